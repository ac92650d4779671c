<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TiXianList.aspx.cs" Inherits="Money_TiXianList" %>
