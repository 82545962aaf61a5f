/*
 * Lists regions from the platform's specific cultures and maps a country's English name to a
 * CountryModel with its phone calling code.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PhoneNumbers;

namespace WeldaVio.Models;

public static class CountryUtils
{
    public static List<RegionInfo> GetCountriesByIso3166()
    {
        var regions = new List<RegionInfo>();
        foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
        {
            var region = new RegionInfo(culture.Name);
            // Several cultures share one region, as en-CA and fr-CA both give CA, so each region
            // is kept once by its two-letter name.
            if (!regions.Any(p => p.Name == region.Name))
            {
                regions.Add(region);
            }
        }
        return regions.OrderBy(p => p.EnglishName).ToList();
    }

    public static CountryModel GetCountryModelByName(string countryName)
    {
        var phoneUtil = PhoneNumberUtil.GetInstance();
        var isoCountry = GetCountriesByIso3166().FirstOrDefault(c => c.EnglishName == countryName);
        // An unmatched name still yields a model, with only CountryName set.
        if (isoCountry == null) return new CountryModel { CountryName = countryName };

        return new CountryModel
        {
            CountryCode = phoneUtil.GetCountryCodeForRegion(isoCountry.TwoLetterISORegionName).ToString(),
            CountryName = isoCountry.EnglishName,
            FlagUrl = isoCountry.TwoLetterISORegionName.ToLower()
        };
    }
}
