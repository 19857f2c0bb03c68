<%@ Page Language="C#" %>
<html><body>
<h1>Świadectwo pracy</h1>
<p>Pracownik: <%= Pracownik.ImięNazwisko %>, PESEL <%= Pracownik.PESEL %></p>
<p>Okres zatrudnienia: <%= PracHistoria.Etat.Okres %>, na dzień <%= Date %></p>
<p>Rodzaj: <%= Int32 %>, przyczyna: <%= String %></p>
</body></html>
