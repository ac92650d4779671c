<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeList.aspx.cs" Inherits="Product_LifeList" %>
<html><body><form id="form1" runat="server">
<input name="user" /><input name="lifeproduct_type" /><input name="lifeproduct_api" /><input name="lifeproduct_province" /><input name="lifeproduct_city" /><input name="keyfield" /><input name="keyword" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
