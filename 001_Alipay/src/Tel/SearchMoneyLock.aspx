<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SearchMoneyLock.aspx.cs" Inherits="Tel_SearchMoneyLock" %>
