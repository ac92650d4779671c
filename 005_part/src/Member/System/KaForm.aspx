<%@ Page Language="C#" AutoEventWireup="true" CodeFile="KaForm.aspx.cs" Inherits="Member_System_KaForm" %>
