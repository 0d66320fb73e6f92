using MisaNor.Core.Extensions;
using MisaNor.Core.Messages;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Strings;
using MisaNor.Core.ViewModels.Orders;
using MvvmCross;
using MvvmCross.ViewModels;
using NodaMoney;
using Refit;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public partial class OrderListSectionSummary : OrderListTemplate
    {
		#region Fields

        private OrderListSectionHeader _sectionHeader;
		private Money _sectionTotal;
		private Money _originalSectionTotal;
		//Percentage discount of section
		private Money _discount;
		//Sum of articles' total (for percentual discount calculation)
		private Money _articleTotal;
		//Original _totalArticleValue needed for correct summary calculation when amountInput TextBox is empty
		private Money _origArticleValue;
        //Free text section = true
		private bool _freeText;
		private bool _displayPrineroText;

		#endregion

		#region Property

		public MisaNor.Core.Wrapper.Orders.Detail.OrderListSectionHeader SectionHeader
        {
            get { return _sectionHeader; }
            set
            {
                _sectionHeader = value;
                RaisePropertyChanged(() => SectionHeader);
            }
        }

        /// <summary>
        /// Gross
        /// </summary>
        public Money SectionTotal
        {
            get
            {
                return _sectionTotal;
            }
            set
            {
                _sectionTotal = value;
                RaisePropertyChanged(() => SectionTotal);
                RaisePropertyChanged(() => SectionValueVisible);
            }
        }

        public bool SectionValueVisible
        {
            get { return SectionTotal != null && SectionTotal.Amount > 0; }
            set { }
        }

		/// <summary>
		/// Sum of articles' total (for percentual discount calculation)
		/// </summary>
		public Money ArticleTotal
		{
			get
			{
				return _articleTotal;
			}
			set
			{
				_articleTotal = value;
				RaisePropertyChanged(() => ArticleTotal);
			}
		}

		/// <summary>
		/// Percentage discount of section
		/// </summary>
		public Money Discount
		{
			get
			{
				return _discount;
			}
			set
			{
				if (_discount == value) return;
				_discount = value;
				SectionTotal = OriginalSectionTotal * (1 - (_discount.Amount * 0.01M));
				_origArticleValue = ArticleTotal;
				RaisePropertyChanged(() => Discount);
            }
        }

		/// <summary>
		/// Only gets raised if the total values will be changed
		/// </summary>
		public Money OriginalSectionTotal
		{
			get { return _originalSectionTotal; }
			set { _originalSectionTotal = value; }
		}

		/// <summary>
		/// Free text section = true
		/// </summary>
		public bool FreeText
		{
			get
			{
				return _freeText;
			}
			set
			{
				_freeText = value;
				RaisePropertyChanged(() => FreeText);
			}
		}

		/// <summary>
		/// Is notice needed
		/// </summary>
		public bool IsPrineroText
		{
			get { 
				return DisplayPrineroText || PrineroText; 
			}
		}

		/// <summary>
		/// If in shopping cart = false
		/// </summary>
		public bool DisplayPrineroText
		{
			get { return _displayPrineroText; }
			set
			{
				_displayPrineroText = value;
				RaisePropertyChanged(() => DisplayPrineroText);
				RaisePropertyChanged(() => IsPrineroText);
			}
		}

		/// <summary>
		/// Section has prinero red articles
		/// </summary>
		public bool PrineroText { get; set; }

		public bool ShowFee { get; set; }
        public string StockValue { get; set; }
		public bool StockValueVisible => !ShowFee && !FreeText;

		public ShoppingCartType CartType { get; set; }

		#endregion

		public OrderListSectionSummary()
        {
        }

		/// <summary>
		/// passed in Section-level absolute discount not applied ConditionalDiscount = null
		/// </summary>
		/// <param name="relevantTotal"></param>
		/// <param name="changedTotalValue"></param>
		public void RecalcTotal(Money relevantTotal, Money changedTotalValue)
		{
			//SectionTotal related recalcs
			SectionTotal += changedTotalValue - relevantTotal;

			RecalcDiscount();
		}

		/// <summary>
		/// recalc after amount inc/decrement save
		/// </summary>
		/// <param name="relevantAmount"></param>
		/// <param name="changedAmount"></param>
		public void RecalcAmountFeeBased(int relevantAmount, int changedAmount)
		{
			// Delta update. The caller must pass the amount that was previously included.
			_totalFeeBasedAmount += changedAmount - relevantAmount;
			RaisePropertyChanged(() => FeeBasedAmount);
		}

		/// <summary>
		/// recalc after free input save
		/// </summary>
		/// <param name="relevantAmount"></param>
		/// <param name="changedAmount"></param>
		public void RecalcAmountFree(int relevantAmount, int changedAmount)
		{
			_totalFreeAmount += changedAmount - relevantAmount;
			RaisePropertyChanged(() => FreeAmount);
		}

		/// <summary>
		/// Recalcs the discounnt of an section (2C +3)
		/// </summary>
		public void RecalcDiscount()
		{
			//ArticleTotal recalcs
			ArticleTotal = OriginalPrice();


			// When the article total falls under a positive section discount, the percentage is
			// re-derived so the section total stays fixed. If the article total rises, the
			// discount is dropped unless it is 100.
			if (((_origArticleValue > ArticleTotal && _origArticleValue.Amount > 0) || ArticleTotal.Amount == 0) && Discount.Amount > 0)
			{
				// For example, an article total of 200 and a section total of 150 give a discount
				// of 25.
				if (SectionTotal.Amount > 0) Discount = 100 - 100 / (ArticleTotal / SectionTotal);
				else Discount = 0;
			}
			else if ((_origArticleValue < ArticleTotal && _origArticleValue.Amount > 0) || (ArticleTotal.Amount > 0 && _origArticleValue.Amount == 0))
			{
				if (SectionTotal.Amount > 0 && Discount.Amount != 100) Discount = 0;
			}
			else if (Discount.Amount == 0)
			{
				SectionTotal = ArticleTotal;
				//Percental discount calcs
				if ((SectionHeader as OrderListSectionHeader).Articles[0] as OrderListArticle != null)
				{
					OrderListArticle article = (SectionHeader as OrderListSectionHeader).Articles[0] as OrderListArticle;
					if (!article.IsPercentalCalculated)
					{
						SectionTotal = SectionTotal * (100 - article.PercentalDiscount) / 100;
					}
				}
			}
			// Becomes the base that Discount's setter scales, so it must be updated after every
			// recalculation.
			OriginalSectionTotal = SectionTotal;
		}

		/// <summary>
		/// Modified article total, because we use NetPrice and not listprice.
		/// </summary>
		/// <returns></returns>
		protected Money OriginalPrice()
		{
			Money orig = Money.Euro(0);

			OrderListSectionHeader section = SectionHeader as OrderListSectionHeader;	

			// Works on a running sum: a percentage reduces everything summed so far, not only this
			// article's share.
			foreach(OrderListArticle article in section.Articles)
			{
				if (article.NetPrice.Amount > 0)
				{
					orig += article.AmountFeeBased * article.NetPrice;
				}
				else
				{
					orig += article.AmountFeeBased * article.GrossPrice;
					if (article.PercentalDiscount > 0)
					{
						orig = orig - (orig * article.PercentalDiscount / 100);
					}
				}
			}

			return orig; // Originalpreis für Rabattberechnung auf Sectionebene
		}

		/// <summary>
		/// Recalcs the Sections Total price if the amount or article changes
		/// </summary>
		public void RecalcPrice()
		{
			ArticleTotal = OriginalPrice();
			SectionTotal = ArticleTotal;
            // Setting Discount to zero rescales from OriginalSectionTotal. That only happens when
            // the discount actually changes, because the setter ignores equal values.
            Discount = Money.Euro(0);
            RaisePropertyChanged(() => SectionTotal);

        }



        public void PercentalDiscountManuallyChanged()
        {
            // Free-text sections keep their section discount.
            if (!FreeText && !_showFree)
                Discount = 0M;
        }
    }
}
