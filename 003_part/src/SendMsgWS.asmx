<%@ WebService Language="C#" Class="SendMsgWS" %>
