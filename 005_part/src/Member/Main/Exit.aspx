<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Exit.aspx.cs" Inherits="Member_Main_Exit" %>
