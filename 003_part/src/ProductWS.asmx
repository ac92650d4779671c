<%@ WebService Language="C#" Class="ProductWS" %>
