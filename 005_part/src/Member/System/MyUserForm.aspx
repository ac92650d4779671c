<%@ Page Language="C#" AutoEventWireup="true" CodeFile="MyUserForm.aspx.cs" Inherits="Member_System_MyUserForm" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
