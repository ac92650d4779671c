<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelPriceInnerList.aspx.cs" Inherits="Product_TelPriceInnerList" %>
<html><body><form id="form1" runat="server">
<input name="telapi" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
