<%@ Page Language="C#" AutoEventWireup="true" CodeFile="DetialList.aspx.cs" Inherits="Member_Money_DetialList" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %><form id="form1" runat="server">
<input name="startdate" /><input name="enddate" /><input name="adtype" /><input name="keyfield" /><input name="keyword" />
<asp:Button ID="btnExplor" runat="server" Text="导出" OnClick="btnExplor_Click" />
</form></body></html>
