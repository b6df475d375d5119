<%@ Application Codebehind="WebApiApplication.cs" Inherits="act.web.api.WebApiApplication" Language="C#" %>
