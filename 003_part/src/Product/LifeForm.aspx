<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeForm.aspx.cs" Inherits="Product_LifeForm" %>
