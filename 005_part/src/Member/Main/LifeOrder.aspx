<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LifeOrder.aspx.cs" Inherits="Member_Main_LifeOrder" %>
