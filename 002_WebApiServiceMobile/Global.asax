<%@ Application Codebehind="Global.asax.cs" Inherits="WebApiServiceMobile.WebApiApplication" Language="C#" %>
