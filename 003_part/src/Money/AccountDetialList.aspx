<%@ Page Language="C#" AutoEventWireup="true" CodeFile="AccountDetialList.aspx.cs" Inherits="Money_AccountDetialList" %>
<html><body><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="keyfield" /><input name="keyword" /><input name="ad_account" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
