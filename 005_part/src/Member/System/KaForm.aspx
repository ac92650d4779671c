<%@ Page Language="C#" AutoEventWireup="true" CodeFile="KaForm.aspx.cs" Inherits="Member_System_KaForm" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
