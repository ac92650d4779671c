<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TiXianForm.aspx.cs" Inherits="Member_Money_TiXianForm" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
