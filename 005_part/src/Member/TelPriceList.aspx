<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelPriceList.aspx.cs" Inherits="Member_TelPriceList" %>
