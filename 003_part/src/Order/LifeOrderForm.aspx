<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeOrderForm.aspx.cs" Inherits="Order_LifeOrderForm" %>
