<%@ Page Language="C#" %>
<html><body>
<h1>Payslip</h1>
<p>Employee: <%= Wyplata.Pracownik.ImięNazwisko %> (<%= Wyplata.Pracownik.Kod %>)</p>
<p>Address: <%= Wyplata.Pracownik[Wyplata.Data].AdresZamieszkania %></p>
<p>Payroll month: <%= Wyplata.ListaPlac.MiesiacZUS %>, paid on <%= Wyplata.Data %></p>
</body></html>
