<%@ Application Inherits="ValsaLia.Web.MvcApplication" Language="C#" %>
