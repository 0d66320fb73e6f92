/*
 * Applies a page of product data from the REST "products" endpoint to local SQLite article rows,
 * and keeps each article's media records in step with the images and video in that payload.
 * Migrate runs inside one transaction. For each product it overwrites the text fields of the
 * matching Article. It then compares the incoming images and video against the stored ArticleMedia
 * rows. New media are inserted and queued for download through SendMediaRequest. Stale ones are
 * queued for deletion and removed from the database. The remaining classes are the Newtonsoft.Json
 * shapes the payload is deserialized into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using Logger = Prinonor.Common.Debugging.Logger;

namespace MisaNor.Core.RestWrapper.Products
{
  /// <summary>
  /// Wrapper for one deserialized products response; its Migrate writes into Article and
  /// ArticleMedia tables that must already exist on the connection.
  /// </summary>
  [Endpoint("products")]
  public class ProductListRestWrapper : BaseRestWrapper<ArticleMedia>
  {
    /// <summary>
    /// Cached after the first successful resolve; stays null if the IoC container has no
    /// registration.
    /// </summary>
    private IArticleMediaService _articleMediaService;

    /// <summary>
    /// Resolves lazily from the MvvmCross IoC provider on first use. While no service is
    /// registered, every access tries the resolve again and returns null.
    /// </summary>
    protected IArticleMediaService ArticleMediaService
    {
      get
      {
        if(_articleMediaService != null)
          return _articleMediaService;

        Mvx.IoCProvider.TryResolve<IArticleMediaService>(out _articleMediaService);
        return _articleMediaService;
      }
    }

    /// <summary>
    /// Products in payload order; Migrate walks this list and throws inside its try block if it is
    /// null, which rolls the transaction back.
    /// </summary>
    [JsonProperty("products")]
    public List<ProductRestWrapper> Products { get; set; }
    /// <summary>
    /// Copied into DocNum of every ArticleMedia row created during Migrate.
    /// </summary>
    [JsonProperty("version")]
    public string Version { get; set; }
    
    /// <summary>
    /// Returns true when every product was applied and the transaction committed. Returns false
    /// after any exception, in which case all article and media changes made in this call are
    /// rolled back. Media downloads or deletions already queued on ArticleMediaService are not
    /// undone by the rollback.
    /// </summary>
    public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
    {
      Logger.Log($"Migrate von Type: {Type} wird ausgeführt");

      bool success = true;
      Stopwatch totalWatch = Stopwatch.StartNew();
      try
      {
        // Progress counter starting point from the base class for this page; it is incremented
        // only for products whose article exists locally.
        int step = GetFirstStep(pageNumber);
        await connection.BeginTransaction();
        
        foreach (var prodcutRestWrapper in Products)
        {
          // On cancellation the updates made so far are committed, not rolled back, and the method
          // returns true without stopping or logging the stopwatch.
          if (SynchronizationService.CancelSync)
          {
            Logger.Log("CancelSync == true; Migrate wird abgebrochen");
            await connection.Commit();
            return success;
          }

          // Products are matched to articles by article number equal to Article.Id; a product with
          // no local article is skipped without progress, media changes or error.
          List<Article> localItems =
            await connection.GetTable<Article>(item => item.Id == prodcutRestWrapper.Number);
          Article localItem = localItems.FirstOrDefault();
          if (localItem == null)
          {
            Logger.Log($"Article mit ID={prodcutRestWrapper.Number} nicht gefunden. Wird übersprungen", Severity.Debug);
            continue;
          }

          synchronizationService.SendProgressNotification<ProductListRestWrapper>(
            new SynchronizationEventArgs("Produkte", ++step, GetActResultCount(), true));

          // The payload is authoritative: if languages or the "de" container is missing, each of
          // these fields is overwritten with null rather than kept.
          localItem.Ean = prodcutRestWrapper.Ean;
          localItem.Longteaser = prodcutRestWrapper.Languages?.LanguageContainer?.Teaser;
          localItem.Subline = prodcutRestWrapper.Languages?.LanguageContainer?.Subline;
          localItem.Body = prodcutRestWrapper.Languages?.LanguageContainer?.Body;
          localItem.Ingredients = prodcutRestWrapper.Languages?.LanguageContainer?.Ingredients;
          localItem.Usage = prodcutRestWrapper.Languages?.LanguageContainer?.Usage;
          localItem.Inci = prodcutRestWrapper.Languages?.LanguageContainer?.Inci;
          localItem.Intro = prodcutRestWrapper.Languages?.LanguageContainer?.Intro;
          localItem.PackagingText = prodcutRestWrapper.Languages?.LanguageContainer?.PackagingText;

          await connection.UpdateItem(localItem);

          if (ArticleMediaService == null)
          {
            Logger.Log($"ArticleMediaService == null", Severity.Warning);
          }
          
          // Snapshot of the media stored before this product's changes. Rows inserted below are
          // not in it, so the removal pass further down only judges pre-existing rows. With no
          // service it is null, and every incoming medium counts as new.
          List<ArticleMedia> localMediae = ArticleMediaService != null ? await ArticleMediaService.GetArticleMediaeForArticle(localItem.Id) : null;

          if (prodcutRestWrapper.Languages != null &&
              prodcutRestWrapper.Languages.LanguageContainer != null &&
              prodcutRestWrapper.Languages.LanguageContainer.Images != null &&
              prodcutRestWrapper.Languages.LanguageContainer.Images.Any())
          {
            foreach (ImageContainer image in prodcutRestWrapper.Languages.LanguageContainer.Images)
            {
              if (image.Small != null)
              {
                Image smallImage = image.Small;
                // Media Id is built as number_url_suffix; for article "1234" and image "a.jpg" it
                // is "1234_a.jpg_small". A missing match gives -1 both from FindIndex and from the
                // null fallback.
                int index = localMediae?.FindIndex(si => si.Id.Equals(prodcutRestWrapper.Number + "_" + smallImage.Url + "_small")) ?? -1;
                if (index < 0)
                {
                  ArticleMedia newSmallImage = new ArticleMedia()
                  {
                    Id = prodcutRestWrapper.Number + "_" + smallImage.Url + "_small",
                    ArticleId = prodcutRestWrapper.Number,
                    Url = smallImage.Url,
                    MediaType = ArticleMediaType.SmallImage,
                    FileSize = smallImage.FileSize,
                    MimeType = smallImage.MimeType,
                    DocNum = Version,
                    Cursor = prodcutRestWrapper.Cursor
                  };

                  // Queued for download before the row is written; SendMediaRequest silently does
                  // nothing when the service is unresolved, but the row is still stored.
                  SendMediaRequest(newSmallImage, true);
                  
                  await connection.UpdateItem(newSmallImage);
                }
              }

              // Same handling as the small variant with the "_large" suffix, so one ImageContainer
              // can yield two separate media rows.
              if (image.Large != null)
              {
                Image largeImage = image.Large;
                int index = localMediae?.FindIndex(si => si.Id.Equals(prodcutRestWrapper.Number + "_" + largeImage.Url + "_large")) ?? -1;
                if (index < 0)
                {
                  ArticleMedia newLargeImage = new ArticleMedia()
                  {
                    Id = prodcutRestWrapper.Number + "_" + largeImage.Url + "_large",
                    ArticleId = prodcutRestWrapper.Number,
                    Url = largeImage.Url,
                    MediaType = ArticleMediaType.LargeImage,
                    FileSize = largeImage.FileSize,
                    MimeType = largeImage.MimeType,
                    DocNum = Version,
                    Cursor = prodcutRestWrapper.Cursor
                  };

                  SendMediaRequest(newLargeImage, true);

                  await connection.UpdateItem(newLargeImage);
                }
              }
            }
          }

          // Only non-blank video links that contain neither "youtube" nor "vimeo" become media
          // rows; the check is a case-sensitive substring test.
          if (prodcutRestWrapper.Languages != null &&
              prodcutRestWrapper.Languages.LanguageContainer != null &&
              !string.IsNullOrWhiteSpace(prodcutRestWrapper.Languages.LanguageContainer.VideoB2B) &&
              !prodcutRestWrapper.Languages.LanguageContainer.VideoB2B.Contains("youtube") &&
              !prodcutRestWrapper.Languages.LanguageContainer.VideoB2B.Contains("vimeo"))
          {
            // Videos are matched on Url instead of Id. The Id of a new video row is the link
            // itself.
            int index = localMediae?.FindIndex(v => v.Url.Equals(prodcutRestWrapper.Languages.LanguageContainer.VideoB2B)) ?? -1;
            if (index < 0)
            {
              ArticleMedia video = new ArticleMedia()
              {
                Id = prodcutRestWrapper.Languages.LanguageContainer.VideoB2B,
                ArticleId = prodcutRestWrapper.Number,
                Url = prodcutRestWrapper.Languages.LanguageContainer.VideoB2B,
                MediaType = ArticleMediaType.Video,
                DocNum = Version,
                Cursor = prodcutRestWrapper.Cursor
              };

              SendMediaRequest(video, true);
              
              await connection.UpdateItem(video);
            }
          }

          // Removal pass over the pre-existing media. A type is only pruned when the payload
          // supplies at least one entry of that type, so a product that arrives without images or
          // video keeps its stored ones.
          if (localMediae != null && localMediae.Any())
          {
            List<Image> smallImages = new List<Image>();
            List<Image> largeImages = new List<Image>();
            if (prodcutRestWrapper.Languages?.LanguageContainer?.Images != null &&
                prodcutRestWrapper.Languages.LanguageContainer.Images.Any())
            {
              foreach (ImageContainer image in prodcutRestWrapper.Languages.LanguageContainer.Images)
              {
                if(image.Small != null)
                  smallImages.Add(image.Small);
                if(image.Large != null)
                  largeImages.Add(image.Large);
              }
            }

            foreach (ArticleMedia localMedia in localMediae)
            {
              bool deleteMediaInDb = false;
              ArticleMedia media = localMedia;
              if (smallImages.Any() && media.MediaType == ArticleMediaType.SmallImage)
              {
                // Rebuilds the same Id format used on insert; a stored small image whose Id
                // matches no incoming small image is stale.
                int index = smallImages.FindIndex(image => (prodcutRestWrapper.Number + "_" + image.Url + "_small").Equals(media.Id));
                if (index < 0)
                {
                  deleteMediaInDb = true;
                  SendMediaRequest(media, false);
                }
              }

              if (largeImages.Any() &&
                  media.MediaType == ArticleMediaType.LargeImage)
              {
                int index = largeImages.FindIndex(image => (prodcutRestWrapper.Number + "_" + image.Url + "_large").Equals(media.Id));
                if (index < 0)
                {
                  deleteMediaInDb = true; 
                  SendMediaRequest(media, false);
                }
              }

              // With a non-blank incoming video, any stored video with a different Url is removed.
              // This also applies when the incoming link is a "youtube" or "vimeo" one that was
              // not itself stored.
              if (!string.IsNullOrWhiteSpace(prodcutRestWrapper.Languages?.LanguageContainer?.VideoB2B) &&
                  media.MediaType == ArticleMediaType.Video)
              {
                if (!prodcutRestWrapper.Languages.LanguageContainer.VideoB2B.Equals(media.Url))
                {
                  deleteMediaInDb = true; 
                  SendMediaRequest(media, false);
                }
              }

              // Each stale row is queued for file deletion above and deleted here once, even if it
              // met more than one condition.
              if (deleteMediaInDb)
              {
                await connection.DeleteItem(media);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // Message and stack trace are logged; any failure aborts the remaining products and
        // triggers the rollback below.
        success = false;
        Logger.Log(e.Message, Severity.Error);
        Logger.Log(e.StackTrace, Severity.Error);
      }

      if (success)
      {
        await connection.Commit();
      }
      else
      {
        await connection.Rollback();
      }

      totalWatch.Stop();
      totalWatch.Log();
      return success;
    }

    /// <summary>
    /// Routes a medium to the service's download queue when download is true, otherwise to its
    /// delete queue; without a resolved service the request is dropped.
    /// </summary>
    private void SendMediaRequest(ArticleMedia media, bool download)
    {
      if (download)
      {
        ArticleMediaService?.AddToDownloadMedia(media);
      }
      else
      {
        ArticleMediaService?.AddToDeleteMedia(media);
      }
    }
  }

  /// <summary>
  /// One product entry of the payload. NullValueHandling.Ignore leaves a property at its default
  /// when the JSON value is null.
  /// </summary>
  public class ProductRestWrapper
  {
    [JsonProperty("articleNumber", NullValueHandling = NullValueHandling.Ignore)]
    public string Number { get; set; }

    [JsonProperty("relatedArticleNumbers", NullValueHandling = NullValueHandling.Ignore)]
    public object[] RelatedArticleNumbers { get; set; }

    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }

    [JsonProperty("ean", NullValueHandling = NullValueHandling.Ignore)]
    public string Ean { get; set; }

    [JsonProperty("manufacturer", NullValueHandling = NullValueHandling.Ignore)]
    public string Manufacturer { get; set; }

    [JsonProperty("materialGroup", NullValueHandling = NullValueHandling.Ignore)]
    public object MaterialGroup { get; set; }

    [JsonProperty("productType", NullValueHandling = NullValueHandling.Ignore)]
    public object ProductType { get; set; }

    [JsonProperty("cursor", NullValueHandling = NullValueHandling.Ignore)]
    public string Cursor { get; set; }

    [JsonProperty("languages", NullValueHandling = NullValueHandling.Ignore)]
    public Languages Languages { get; set; }
  }

  /// <summary>
  /// Only the "de" language entry is read; other language keys in the JSON are ignored.
  /// </summary>
  public class Languages
  {
    [JsonProperty("de", NullValueHandling = NullValueHandling.Ignore)]
    public De LanguageContainer { get; set; }
  }

  /// <summary>
  /// German language content; Migrate copies most text fields to the article, and Images and
  /// VideoB2B drive the media sync.
  /// </summary>
  public class De
  {
    [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
    public string Label { get; set; }

    [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
    public string Title { get; set; }

    [JsonProperty("subtitle", NullValueHandling = NullValueHandling.Ignore)]
    public string Subtitle { get; set; }

    [JsonProperty("subline", NullValueHandling = NullValueHandling.Ignore)]
    public string Subline { get; set; }

    [JsonProperty("teaser", NullValueHandling = NullValueHandling.Ignore)]
    public string Teaser { get; set; }

    [JsonProperty("intro", NullValueHandling = NullValueHandling.Ignore)]
    public string Intro { get; set; }

    [JsonProperty("body", NullValueHandling = NullValueHandling.Ignore)]
    public string Body { get; set; }

    [JsonProperty("description_b2b", NullValueHandling = NullValueHandling.Ignore)]
    public string DescriptionB2B { get; set; }

    [JsonProperty("video_b2b", NullValueHandling = NullValueHandling.Ignore)]
    public string VideoB2B { get; set; }

    [JsonProperty("usage", NullValueHandling = NullValueHandling.Ignore)]
    public string Usage { get; set; }

    [JsonProperty("ingredients", NullValueHandling = NullValueHandling.Ignore)]
    public string Ingredients { get; set; }

    [JsonProperty("inci", NullValueHandling = NullValueHandling.Ignore)]
    public string Inci { get; set; }
    
    [JsonProperty("packaging", NullValueHandling = NullValueHandling.Ignore)]
    public string Packaging { get; set; }

    [JsonProperty("packaging_text", NullValueHandling = NullValueHandling.Ignore)]
    public string PackagingText { get; set; }
    
    [JsonProperty("images", NullValueHandling = NullValueHandling.Ignore)]
    public ImageContainer[] Images { get; set; }
  }

  /// <summary>
  /// Either size may be absent; Migrate checks each for null separately.
  /// </summary>
  public class ImageContainer
  {
    [JsonProperty("large", NullValueHandling = NullValueHandling.Ignore)]
    public Image Large { get; set; }

    [JsonProperty("small", NullValueHandling = NullValueHandling.Ignore)]
    public Image Small { get; set; }
  }

  public class Image
  {
    /// <summary>
    /// Filled from the JSON "name" key; Migrate uses it both as the media Url and inside the media
    /// Id.
    /// </summary>
    [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
    public string Url { get; set; }

    [JsonProperty("width", NullValueHandling = NullValueHandling.Ignore)]
    public int Width { get; set; }

    [JsonProperty("height", NullValueHandling = NullValueHandling.Ignore)]
    public int Height { get; set; }

    /// <summary>
    /// Value types stay 0 when the JSON value is null or absent; FileSize is stored on the media
    /// row as is.
    /// </summary>
    [JsonProperty("filesize", NullValueHandling = NullValueHandling.Ignore)]
    public int FileSize { get; set; }

    [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
    public string MimeType { get; set; }

    [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
    public string Description { get; set; }

    [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
    public string Label { get; set; }

    [JsonProperty("res", NullValueHandling = NullValueHandling.Ignore)]
    public int Res { get; set; }

    [JsonProperty("resUnit", NullValueHandling = NullValueHandling.Ignore)]
    public string ResUnit { get; set; }
  }
}
