<%@ Control Language="C#" Inherits="controls_module_communication" %>
