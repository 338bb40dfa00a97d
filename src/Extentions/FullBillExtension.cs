/*
 * Builds the branding lines that wrap a receipt sent to the Dojo terminal, one sequence for the
 * top and one for the bottom. Both read their values from the DojoPlugin.Default settings and emit
 * a line only for a setting that has a value, so an unconfigured install still yields the fixed
 * separator lines. The footer also asks the host for the restaurant record to print its tax
 * number. Both methods are iterators, so nothing is read until the caller enumerates, and each
 * enumeration reads the settings, the logo file and the restaurant again.
 */
using Dojo.Net.EPOS.Server.Schema;
using Resto.Front.Api.DojoPaymentPlugin.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Front.Api.DojoPaymentPlugin.Extentions
{
    internal static class FullBillExtension
    {
        /// <summary>
        /// Yields lines in a fixed order: logo, merchant name, phone, email, address, header text,
        /// then a single horizontal rule. The rule is emitted even when every setting is empty.
        /// </summary>
        public static IEnumerable<IReceiptLine> GetHeaderReceiptLines()
        {
            if (!string.IsNullOrEmpty(DojoPlugin.Default.LogoPath))
            {
                string logoSVG = string.Empty;
                // A missing or unreadable logo file is logged and the logo line is skipped rather
                // than ending the sequence, so the remaining header lines still follow.
                try
                {
                    logoSVG = File.ReadAllText(DojoPlugin.Default.LogoPath);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Can't read logo file", ex);
                }
                if (!string.IsNullOrEmpty(logoSVG))
                {
                    yield return new ReceiptLineLogo(new ReceiptLogo()
                    {
                        SvgImage = logoSVG
                    });
                }
            }

            // Unlike the other checks here, a merchant name made only of whitespace is treated as
            // absent.
            if (!string.IsNullOrWhiteSpace(DojoPlugin.Default.MerchantName))
            {
                yield return new ReceiptLIneMerchantName(new ReceiptMerchantName()
                {
                    MerchantName = DojoPlugin.Default.MerchantName
                });
            }

            if (!string.IsNullOrEmpty(DojoPlugin.Default.PhoneNumber))
            {
                yield return new ReceiptLineMerchantPhoneNumber(new ReceiptMerchantPhoneNumber()
                {
                    PhoneNumber = DojoPlugin.Default.PhoneNumber
                });
            }

            if (!string.IsNullOrEmpty(DojoPlugin.Default.EmailAddress))
            {
                yield return new ReceiptLineMerchantEmailAddress(new ReceiptMerchantEmailAddress()
                {
                    EmailAddress = DojoPlugin.Default.EmailAddress
                });
            }

            // The postcode is sent only together with at least one address line, so a postcode
            // with no address lines is not printed.
            if (DojoPlugin.Default.AddressLines.Count > 0)
            {
                yield return new ReceiptLineMerchantAddress(new ReceiptMerchantAddress()
                {
                    AddressLines = DojoPlugin.Default.AddressLines.Cast<string>().ToList(),
                    Postcode = DojoPlugin.Default.Postcode
                });
            }

            if (!string.IsNullOrEmpty(DojoPlugin.Default.ReceiptHeaderLineText))
            {
                yield return new ReceiptLineText(new ReceiptText()
                {
                    Value = DojoPlugin.Default.ReceiptHeaderLineText,
                    Size = ReceiptTextSize.Header2,
                    Align = ReceiptTextAlign.Center
                });
            }

            yield return new ReceiptLineHorizontalLine(new ReceiptHorizontalLine()
            {
                Type = ReceiptHorizontalLineType.Single
            });
        }

        /// <summary>
        /// Starts with a double rule, which is always emitted, then the optional footer text, link
        /// caption text, the link itself and the VAT number, in that order.
        /// </summary>
        public static IEnumerable<IReceiptLine> GetFooterReceiptLines()
        {
            yield return new ReceiptLineHorizontalLine(new ReceiptHorizontalLine()
            {
                Type = ReceiptHorizontalLineType.Double
            });

            if (!string.IsNullOrEmpty(DojoPlugin.Default.ReceiptFooterLineText))
            {
                yield return new ReceiptLineText(new ReceiptText()
                {
                    Value = DojoPlugin.Default.ReceiptFooterLineText,
                    Size = ReceiptTextSize.Body,
                    Align = ReceiptTextAlign.Center
                });
            }

            if (!string.IsNullOrEmpty(DojoPlugin.Default.ReceiptUrlLineText))
            {
                yield return new ReceiptLineText(new ReceiptText()
                {
                    Value = DojoPlugin.Default.ReceiptUrlLineText,
                    Size = ReceiptTextSize.Body,
                    Align = ReceiptTextAlign.Center
                });
            }

            if (!string.IsNullOrEmpty(DojoPlugin.Default.ReceiptUrl))
            {
                string description = DojoPlugin.Default.ReceiptUrlDescription;
                // Descriptions longer than 28 characters are cut to their first 28, so a
                // 40-character description keeps characters 0 to 27.
                if (!string.IsNullOrEmpty(description) && description.Length > 28)
                {
                    description = description.Substring(0, 28);
                }

                yield return new ReceiptLineUrl(new ReceiptUrl
                {
                    Url = DojoPlugin.Default.ReceiptUrl,
                    Description = description,
                    ShowQR = DojoPlugin.Default.ReceiptUrlShowQR,
                    ShowURL = DojoPlugin.Default.ReceiptUrlShowURL
                });
            }

            // The VAT line comes from the host restaurant's TaxId, not from plugin settings, and
            // is skipped when that value is empty.
            var restaurant = PluginContext.Operations.GetHostRestaurant();

            if (!string.IsNullOrEmpty(restaurant.TaxId))
            {
                yield return new ReceiptLineVATNumber(new ReceiptVATNumber()
                {
                    VATNumber = restaurant.TaxId
                });
            }
        }
    }
}
