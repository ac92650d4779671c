<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelPriceInnerForm.aspx.cs" Inherits="Product_TelPriceInnerForm" %>
