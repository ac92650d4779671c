<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ReturnUrl.aspx.cs" Inherits="Bank_gopay_ReturnUrl" %>
