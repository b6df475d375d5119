<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>Web API</title></head>
<body>
  <h1>Web API</h1>
  <p>The CRM records over REST. Sign on at <code>POST authorize</code> with Basic credentials and the
     <code>Act-Server-Name</code> and <code>Act-Database-Name</code> headers; send the token it returns as
     <code>Authorization: Bearer &lt;token&gt;</code> to the <code>api/...</code> routes.</p>
  <ul>
    <li><a href="swagger/docs/v1">The routes (Swagger 2.0)</a></li>
    <li><a href="OData/Index">Query options</a></li>
    <li><a href="ActHooks/Index">Webhooks</a></li>
    <li><a href="api/system">System version</a></li>
  </ul>
</body>
</html>
