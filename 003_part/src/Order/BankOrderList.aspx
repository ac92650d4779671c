<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BankOrderList.aspx.cs" Inherits="Order_BankOrderList" %>
<html><body><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="bankorder_statu" /><input name="keyfield" /><input name="keyword" /><input name="bankorder_api" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
