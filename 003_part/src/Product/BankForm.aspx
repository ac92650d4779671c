<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BankForm.aspx.cs" Inherits="Product_BankForm" %>
