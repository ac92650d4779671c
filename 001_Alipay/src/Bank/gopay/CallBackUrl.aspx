<%@ Page Language="C#" AutoEventWireup="true" CodeFile="CallBackUrl.aspx.cs" Inherits="Bank_gopay_CallBackUrl" %>
