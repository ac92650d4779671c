<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BankApiForm.aspx.cs" Inherits="Api_BankApiForm" %>
