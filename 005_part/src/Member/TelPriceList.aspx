<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelPriceList.aspx.cs" Inherits="Member_TelPriceList" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
