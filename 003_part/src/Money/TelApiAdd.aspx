<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelApiAdd.aspx.cs" Inherits="Money_TelApiAdd" %>
