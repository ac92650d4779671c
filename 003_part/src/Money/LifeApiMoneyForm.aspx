<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeApiMoneyForm.aspx.cs" Inherits="Money_LifeApiMoneyForm" %>
