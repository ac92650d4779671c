<%@ Page Language="C#" AutoEventWireup="true" CodeFile="UserList.aspx.cs" Inherits="System_UserList" %>
<html><body><form id="form1" runat="server">
<input name="keyfield" /><input name="keyword" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
