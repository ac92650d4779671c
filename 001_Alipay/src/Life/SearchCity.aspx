<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SearchCity.aspx.cs" Inherits="Life_SearchCity" %>
