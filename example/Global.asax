<%@ Application Language="C#" Inherits="ExampleHost.Global" %>
