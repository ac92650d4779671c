<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeCity.aspx.cs" Inherits="Search_LifeCity" %>
