<%@ Page Language="C#" %>
<html><body>
<h1>Formularz pocztowy</h1>
<p>Adresat: <%= Pracownik.ImięNazwisko %></p>
<p>Adres: <%= PracHistoria.AdresDoKorespondencji %></p>
</body></html>
