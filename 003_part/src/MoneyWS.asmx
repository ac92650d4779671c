<%@ WebService Language="C#" Class="MoneyWS" %>
