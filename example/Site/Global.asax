<%@ Application Inherits="Shop.ShopApplication" Language="C#" %>
