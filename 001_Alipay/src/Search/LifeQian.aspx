<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeQian.aspx.cs" Inherits="Search_LifeQian" %>
