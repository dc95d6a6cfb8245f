<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AdminLogin_Public.aspx.cs" Inherits="Elrorex.AdminLogin_Public" %>
