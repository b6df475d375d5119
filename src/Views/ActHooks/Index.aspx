<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>Web API - Webhooks</title></head>
<body>
  <h1>Webhooks</h1>
  <p>Register a callback URL for the record events you want to hear of with <code>POST api/webhooks</code>;
     list, change, suspend, continue and delete registrations under <code>api/webhooks/{id}</code>.</p>
  <p><a href="../">Back</a></p>
</body>
</html>
