<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>Web API - Query options</title></head>
<body>
  <h1>Query options</h1>
  <p>The list routes take OData query options:</p>
  <ul>
    <li><code>$filter</code>: <code>eq ne gt ge lt le</code>, <code>and or</code>, <code>contains startswith endswith</code>, <code>null</code>;
        for example <code>api/contacts?$filter=lastName eq 'Smith'</code></li>
    <li><code>$orderby</code>: <code>api/contacts?$orderby=lastName desc</code></li>
    <li><code>$top</code> and <code>$skip</code>: a page of the results; the <code>Act-Resource-Pages</code> and
        <code>Act-Resource-Totals</code> headers give the number of pages and records.</li>
  </ul>
  <p><a href="../">Back</a></p>
</body>
</html>
