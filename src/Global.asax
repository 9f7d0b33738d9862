<%@ Application Codebehind="Global.asax.cs" Inherits="Renrilix.Partners.Api.WebApiApplication" Language="C#" %>
