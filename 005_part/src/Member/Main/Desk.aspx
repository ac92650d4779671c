<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Desk.aspx.cs" Inherits="Member_Main_Desk" %>
