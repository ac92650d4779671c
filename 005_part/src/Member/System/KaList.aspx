<%@ Page Language="C#" AutoEventWireup="true" CodeFile="KaList.aspx.cs" Inherits="Member_System_KaList" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
