<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeApiDetialList.aspx.cs" Inherits="Money_LifeApiDetialList" %>
<html><body><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="keyfield" /><input name="keyword" /><input name="lifeapi" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
