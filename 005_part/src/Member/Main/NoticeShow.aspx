<%@ Page Language="C#" AutoEventWireup="true" CodeFile="NoticeShow.aspx.cs" Inherits="Member_Main_NoticeShow" %>
<html><body><%=user_name %> <%=user_code %> <%=config_moneyadd %> <%=config_moneyaddtaobao %></body></html>
