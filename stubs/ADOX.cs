// Stand-in for the ADOX COM interop assembly (ADO Extensions, Windows only), which the import and
// compare forms import as App.Data.Designer.Common.ADOX. They use none of its members, so the
// namespace is all that stands in for it.
namespace App.Data.Designer.Common.ADOX
{
}
