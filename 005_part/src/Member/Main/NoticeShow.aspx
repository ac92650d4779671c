<%@ Page Language="C#" AutoEventWireup="true" CodeFile="NoticeShow.aspx.cs" Inherits="Member_Main_NoticeShow" %>
