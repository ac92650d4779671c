<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelApiDetialList.aspx.cs" Inherits="Money_TelApiDetialList" %>
<html><body><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="keyfield" /><input name="keyword" /><input name="telapi" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
