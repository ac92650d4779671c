<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BankApiTX.aspx.cs" Inherits="Money_BankApiTX" %>
