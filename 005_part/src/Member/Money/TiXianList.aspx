<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TiXianList.aspx.cs" Inherits="Member_Money_TiXianList" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
