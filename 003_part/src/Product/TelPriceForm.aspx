<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelPriceForm.aspx.cs" Inherits="Product_TelPriceForm" %>
