<%@ WebService Language="C#" Class="Telvovio.WsDms.Server.WsDms, Telvovio.WsDms.Server" %>
