/*
 * Narrows queries of property, financial-unit and company rows to those a security module reports
 * as visible, by adding a Where clause that calls the module's IsVisible for each element; the
 * query is deferred, so the module is consulted only when the query is enumerated.
 */
using System.Linq;
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.SecurityModules;

namespace BririZa.Legacy.Security.Extensions
{
    public static class SecurityExtensions
    {
        public static IQueryable<IEjendom> ApplyEjendomSecurity(this IQueryable<IEjendom> query, SecEjendom secEjendom)
        {
            return query.Where(c => secEjendom.IsVisible(c.SelskabNr, c.EjendomNr));
        }

        public static IQueryable<IFinansEnhed> ApplyFinansEnhedSecurity(this IQueryable<IFinansEnhed> query, SecFinansEnhed secFinansEnhed)
        {
            return query.Where(c => secFinansEnhed.IsVisible(c.FinSelskabNr));
        }

        public static IQueryable<ISelskab> ApplySelskabSecurity(this IQueryable<ISelskab> query, SecEjendom secEjendom)
        {
            return query.Where(c => secEjendom.IsVisible(c.SelskabNr));
        }
    }
}
