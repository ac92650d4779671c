<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelPriceList.aspx.cs" Inherits="Product_TelPriceList" %>
<html><body><form id="form1" runat="server">
<input name="user" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
