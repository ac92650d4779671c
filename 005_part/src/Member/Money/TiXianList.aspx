<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TiXianList.aspx.cs" Inherits="Member_Money_TiXianList" %>
