<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SearchCompany.aspx.cs" Inherits="Life_SearchCompany" %>
