<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeOrder.aspx.cs" Inherits="Member_Main_LifeOrder" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
