<%@ Page Language="C#" AutoEventWireup="true" CodeFile="CallBackUrl.aspx.cs" Inherits="Bank_e138_CallBackUrl" %>
