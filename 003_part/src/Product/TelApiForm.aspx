<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelApiForm.aspx.cs" Inherits="Product_TelApiForm" %>
