<%@ Page Language="C#" %>
<%-- The remoting gateway's address, as FluorineFx had it: Web.config (system.web/httpHandlers) maps POST Gateway.aspx to
     FluorineFx.Gateway (stubs/FluorineFx/Gateway.cs). The file stands so that the MVC route does not take the path. --%>
