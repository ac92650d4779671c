<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeOrderList.aspx.cs" Inherits="Order_LifeOrderList" %>
<html><body><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="lifeorder_statu" /><input name="keyfield" /><input name="keyword" /><input name="lifeorder_api" /><input name="lifeorder_type" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
