/*
 * Wraps a native library and runs one-time checks on this assembly. RegisterModule passes the
 * assembly's path to native code. CheckProcessModules finds the loaded module for that path and
 * sends its base address to VerifyModule. If the library is missing, it tries
 * VerifyModuleFallback, then shows a message and exits. Static flags limit each step to one run
 * per process, and the string helpers decode embedded values.
 */
namespace Licensing {
  using System;
  using System.Diagnostics;
  using System.Data;
  using System.Text;
  using System.Runtime.InteropServices;
  using System.Reflection;
  using System.Windows.Forms;

  internal class NativeGuard {
    /// <summary>
    /// Set before the guarded work runs, so a later call returns at once even if the first one
    /// failed.
    /// </summary>
    private static bool messageShown=false;
    private static bool moduleRegistered=false;
    private static bool modulesChecked=false;
    /// <summary>
    /// ExactSpelling makes the loader look up the entry name exactly as given, with no A or W
    /// suffix. CharSet.Ansi marshals the string as a narrow char pointer.
    /// </summary>
    [PreserveSig]
    [DllImport("CyriFen_nat.dll", EntryPoint="k", ExactSpelling=true, CharSet=CharSet.Ansi, SetLastError=true)]
    public static extern bool VerifyModuleFallback(string p0, int p1);
    [PreserveSig]
    [DllImport("CyriFen_nat.dll", EntryPoint="ABqO", ExactSpelling=true, CharSet=CharSet.Ansi, SetLastError=true)]
    public static extern bool VerifyModule(string p0, int p1);
    [PreserveSig]
    [DllImport("CyriFen_nat.dll", EntryPoint="ACWk3", ExactSpelling=true, CharSet=CharSet.Ansi, SetLastError=true)]
    public static extern void RegisterNativeModule(string p0);
    internal static void RegisterModule() {
      if (!NativeGuard.moduleRegistered) {
        NativeGuard.moduleRegistered=true;
        NativeGuard.RegisterNativeModule(typeof(Licensing.NativeGuard).Assembly.Location);
      }
    }

    internal static void SetLockState(bool c) {
    }

    /// <summary>
    /// Casting to byte keeps only the low 8 bits before subtracting from 255. For example, 'A' (65)
    /// becomes (char)190. Applying it twice restores any string whose chars are all below 256.
    /// </summary>
    internal static string ComplementString(string c) {
      string s="";
      int index=0;
      for (; index<c.Length; index++) {
        s=(s+((char)(255-((byte)c[index]))));
      }
      return s;
    }

    /// <summary>
    /// Reads the bytes as UTF-16 little-endian, two bytes per char. Invalid Base64 throws
    /// FormatException.
    /// </summary>
    internal static string DecodeBase64(string c) {
      byte[] s=Convert.FromBase64String(c);
      return Encoding.Unicode.GetString(s, 0, s.Length);
    }

    internal static void ShowLockMessage() {
      if (!NativeGuard.messageShown) {
        NativeGuard.messageShown=true;
        try {
          MessageBox.Show("", "Lock System");
        } catch (System.Exception) {
        }
      }
    }

    internal static void CheckProcessModules() {
      if (!NativeGuard.modulesChecked) {
        NativeGuard.modulesChecked=true;
        string c=typeof(Licensing.NativeGuard).Assembly.Location.ToString();
        int s=0;
        Process process=Process.GetCurrentProcess();
        int index=0;
        // The module whose file name equals this assembly's location gives the base address passed
        // to native code.
        for (; index<process.Modules.Count; index++) {
          try {
            if (process.Modules[index].FileName.ToString()==c.ToString()) {
              s=process.Modules[index].BaseAddress.ToInt32();
              try {
                bool verified=Licensing.NativeGuard.VerifyModule(c, s);
              } catch (System.DllNotFoundException) {
                // A missing primary library moves on to the fallback entry point, and only a
                // second DllNotFoundException reaches the exit path.
                try {
                  bool fallbackVerified=Licensing.NativeGuard.VerifyModuleFallback(c, s);
                } catch (System.DllNotFoundException) {
                  try {
                    MessageBox.Show("Can't find native library!  Please install the " + " native library to your local" + " directory or to your system(32) directory.", "'CyriFen_nat.dll' not found!");
                    Application.Exit();
                    Application.DoEvents();
                  } catch (System.Exception) {
                  }
                }
              }
              // Stops after the first matching module, so verification runs at most once.
              break;
            }
          } catch (System.DllNotFoundException) {
          }
        }
      }
    }
  }
}
