<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelOrderForm.aspx.cs" Inherits="Order_TelOrderForm" %>
