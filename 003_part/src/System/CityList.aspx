<%@ Page Language="C#" AutoEventWireup="true" CodeFile="CityList.aspx.cs" Inherits="System_CityList" %>
