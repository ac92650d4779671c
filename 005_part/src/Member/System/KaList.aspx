<%@ Page Language="C#" AutoEventWireup="true" CodeFile="KaList.aspx.cs" Inherits="Member_System_KaList" %>
