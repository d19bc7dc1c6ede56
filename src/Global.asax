<%@ Application Codebehind="Global.asax.cs" Inherits="HandymanAPI.WebApiApplication" Language="C#" %>
