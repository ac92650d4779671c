<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Desk.aspx.cs" Inherits="Member_Main_Desk" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
