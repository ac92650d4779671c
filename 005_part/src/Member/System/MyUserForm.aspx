<%@ Page Language="C#" AutoEventWireup="true" CodeFile="MyUserForm.aspx.cs" Inherits="Member_System_MyUserForm" %>
