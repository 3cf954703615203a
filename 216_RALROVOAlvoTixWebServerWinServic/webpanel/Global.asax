<%@ Application Language="C#" %>
<%@ Import Namespace="RALROVO.AlvoTix.WebServer.Handlers" %>
<script runat="server">
	void Application_Start(object sender, EventArgs e) { GlobalImplementation.ApplicationStart(this); }
	void Application_End(object sender, EventArgs e) { GlobalImplementation.ApplicationEnd(this); }
</script>
