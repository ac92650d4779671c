<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ReportZCFZ.aspx.cs" Inherits="Money_ReportZCFZ" %>
