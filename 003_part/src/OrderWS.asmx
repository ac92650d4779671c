<%@ WebService Language="C#" Class="OrderWS" %>
