<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BankApiList.aspx.cs" Inherits="Api_BankApiList" %>
