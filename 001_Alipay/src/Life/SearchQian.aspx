<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SearchQian.aspx.cs" Inherits="Life_SearchQian" %>
