<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ProvinceForm.aspx.cs" Inherits="System_ProvinceForm" %>
