<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SearchProvince.aspx.cs" Inherits="Life_SearchProvince" %>
