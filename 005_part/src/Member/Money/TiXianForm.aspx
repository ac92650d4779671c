<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TiXianForm.aspx.cs" Inherits="Member_Money_TiXianForm" %>
