<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SearchMoneyLock.aspx.cs" Inherits="Life_SearchMoneyLock" %>
