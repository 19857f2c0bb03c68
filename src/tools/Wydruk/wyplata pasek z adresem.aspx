<%@ Page Language="C#" %>
<html><body>
<h1>Pasek wypłaty</h1>
<p>Pracownik: <%= Wyplata.Pracownik.ImięNazwisko %> (<%= Wyplata.Pracownik.Kod %>)</p>
<p>Adres: <%= Wyplata.Pracownik[Wyplata.Data].AdresZamieszkania %></p>
<p>Lista płac: <%= Wyplata.ListaPlac.Numer %>, wypłata z dnia <%= Wyplata.Data %></p>
</body></html>
