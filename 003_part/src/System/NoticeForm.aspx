<%@ Page Language="C#" AutoEventWireup="true" CodeFile="NoticeForm.aspx.cs" Inherits="System_NoticeForm" %>
