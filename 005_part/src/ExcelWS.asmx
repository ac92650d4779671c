<%@ WebService Language="C#" Class="ExcelWS" %>
