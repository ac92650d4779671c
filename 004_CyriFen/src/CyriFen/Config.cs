/*
 * Builds settings from the application's appSettings as soon as a Config is constructed. When the
 * configuration file name matches, it decrypts a license value and rejects the request if the
 * lowercased host is not in that text or its expiry has passed. Either way it then reads two
 * settings. Any exception is stored in Err.ErrString instead of being thrown.
 */
namespace CyriFen {
  using System;
  using System.Configuration;
  using Licensing;

  public class Config {
    private string primarySetting;

    private string secondarySetting;

    private string licenseData;

    /// <summary>
    /// Each read creates a new Config, so Load and its license check run again on every access.
    /// </summary>
    public static Config Instance {
      get {
        return new Config();
      }
    }

    public Config() {
      this.Load();
    }

    internal string PrimarySetting {
      set {
        this.primarySetting=value;
      }
      get {
        return this.primarySetting;
      }
    }

    internal string SecondarySetting {
      set {
        this.secondarySetting=value;
      }
      get {
        return this.secondarySetting;
      }
    }

    internal string LicenseData {
      set {
        this.licenseData=value;
      }
      get {
        return this.licenseData;
      }
    }

    private void Load() {
      try {
        if (AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.EndsWith(Licensing.NativeGuard.DecodeBase64(""))) {
          // The decrypted license text is later searched for the host name and split on
          // semicolons, so it must hold both.
          this.LicenseData=AES.DES3Decrypt(ConfigurationManager.AppSettings[Licensing.NativeGuard.DecodeBase64("")], Licensing.NativeGuard.DecodeBase64("cwB3ADEAMwAyADUAOAA2AA=="), Licensing.NativeGuard.DecodeBase64("MQAzADIANQA4ADYA"), Licensing.NativeGuard.DecodeBase64("YwBuAHMAaABpAHQAbwB1AA=="));
          string c="";
          string s=Licensing.NativeGuard.DecodeBase64("U19NUt9XDVQ=");
          c=Utils.Request.Url.DnsSafeHost.ToLower();
          // On a match the CPU info replaces the host with a different message prefix, and this
          // branch skips the license and expiry checks.
          if (c.ToLower().Contains(Licensing.NativeGuard.DecodeBase64(""))) {
            c=Utils.GetCpuInfo();
            s=Licensing.NativeGuard.DecodeBase64("U19NUjpnaFb3Uw==");
          } else {
            if (!this.LicenseData.Contains(c)) {
              Utils.Response.Write(Licensing.NativeGuard.DecodeBase64("")+s+Licensing.NativeGuard.DecodeBase64("Gv8=")+c);
              Utils.Response.End();
            }
            string[] parts=this.LicenseData.Split(new char[]{';'});
            // For "host;2030-01-01" parts[1] is the expiry date. A missing second field or a past
            // date rejects the request, and an unparsable date throws into the catch below.
            if (parts.Length<=1||Convert.ToDateTime(parts[1])<DateTime.Now) {
              Utils.Response.Write(Licensing.NativeGuard.DecodeBase64("")+s+Licensing.NativeGuard.DecodeBase64("Gv8=")+c);
              Utils.Response.End();
            }
          }
        }
        this.PrimarySetting = ConfigurationManager.AppSettings[Licensing.NativeGuard.DecodeBase64("")];
        this.SecondarySetting = ConfigurationManager.AppSettings[Licensing.NativeGuard.DecodeBase64("UAByAG8AdgBpAGQAZQByAA==")];
      } catch (Exception ex) {
        // If Load throws before the last two assignments, PrimarySetting and SecondarySetting stay
        // null.
        Err.ErrString=ex.ToString();
      }
    }
  }
}
