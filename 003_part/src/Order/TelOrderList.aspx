<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelOrderList.aspx.cs" Inherits="Order_TelOrderList" %>
<html><body><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="telorder_statu" /><input name="keyfield" /><input name="keyword" /><input name="telorder_api" /><input name="telorder_operators" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
