<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TelApiList.aspx.cs" Inherits="Api_TelApiList" %>
