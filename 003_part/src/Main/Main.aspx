<%@ Page Language="C#" AutoEventWireup="true" Inherits="ManagerBase" %>
