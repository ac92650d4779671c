<%@ WebService Language="C#" Class="WSHelp" %>
